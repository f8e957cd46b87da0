/*
 * Lets the owning client choose a structure from the tile-content database and place it on, or
 * remove it from, tiles of its own planet's hex sphere, while the server checks cost and space. It
 * runs as an action on an action stack. Awake disables the component and OnBegin enables it, so
 * OnEnable then builds a new HexPlacementSystem, hooks the primary, secondary and rotate inputs to
 * it and turns on the BuildMode action map; OnInterrupt and OnFinish disable it, which undoes
 * that. Each update the owner asks the server through RequestPlacementValidationServerRpc to check
 * the hovered tile. The server writes the verdict into the replicated netIsValidPlacement flag,
 * which switches the ghost's material and gates PlaceCurrent.
 */
using System;
using System.Linq;

using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime.ActionStacks;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    public partial class BuildMode : NetActionBehaviour, INetworkPlayerComponent
    {
        internal static readonly DLogCategory LogCategory = new DLogCategory("BuildController", Color.green);

        /// <summary>
        /// Written by the server in ValidatePlacement and read on the owner. With Netcode's default
        /// permissions only the server may write it, and the owner sees each result a network round
        /// trip after asking.
        /// </summary>
        private readonly NetworkVariable<bool> netIsValidPlacement = new NetworkVariable<bool>();

        #region Variables

        [field: Header("GUI Icons")]
        [field: SerializeField] internal Sprite BuildIcon { get; private set; }
        [field: SerializeField] internal Sprite RemoveIcon { get; private set; }

        [SerializeField] private Material ghostMaterial;
        [SerializeField] private Material ghostInvalidMaterial;
        [SerializeField] private Material debugSphereMaterial;

        /// <summary>
        /// Set together with currentStructurePrefab in SelectStructure; a null prefab means nothing
        /// is selected yet.
        /// </summary>
        private TileContentID currentStructureId;
        private NetworkTileContentBase currentStructurePrefab;

        /// <summary>
        /// Created again on every owner enable, so it stays null on the server and on non-owners.
        /// </summary>
        private HexPlacementSystem placementSystem;
        private TileContentDatabase structureDatabase;
        private HexSphere.HexSphere targetPlanetSphere;

        /// <summary>
        /// Set only when this instance is owner or server; ValidatePlacement and RefundResources
        /// use its resources on the server.
        /// </summary>
        private NetworkPlayer player;

        #endregion

        #region Public Properties

        public bool IsValidPlacement => netIsValidPlacement.Value;
        public Material DebugSphereMaterial => debugSphereMaterial;
        public TileContentData CurrentStructureData { get; private set; }
        #endregion

        #region Events

        public event Action<TileContentData> OnStructureSelected;

        #endregion

        #region Unity Callbacks

        /// <summary>
        /// Starting disabled means OnEnable's input setup first runs when OnBegin enables the
        /// component.
        /// </summary>
        private void Awake()
        {
            enabled = false;
            structureDatabase = Database<TileContentDatabase, TileContentID, TileContentData, TileContentDefinition>.Instance;
        }

        /// <summary>
        /// Looks up the planet sphere by OwnerClientId. On clients that are neither owner nor
        /// server, the sphere and player stay null.
        /// </summary>
        public void Initialize(NetworkPlayer player)
        {
            if (IsOwner || IsServer)
            {
                targetPlanetSphere = PlayerManager.Instance.GetPlayerPlanet(OwnerClientId).HexSphere;
                enabled = false;

                this.player = player;
            }
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
        }

        /// <summary>
        /// Enabling here runs OnEnable, and IsDone false marks the action as still in progress.
        /// </summary>
        public override void OnBegin()
        {
            base.OnBegin();
            enabled = true;
            IsDone = false;
        }

        /// <summary>
        /// Interrupt and finish behave the same: disabling runs OnDisable, which removes the ghost,
        /// the callbacks and the action map.
        /// </summary>
        public override void OnInterrupt()
        {
            base.OnInterrupt();
            enabled = false;
            IsDone = true;
        }

        public override void OnFinish()
        {
            base.OnFinish();
            enabled = false;
            IsDone = true;
        }

        private void OnEnable()
        {
            // Only the spawned owner drives input and the ghost; on the server or a non-owner,
            // enabling does nothing.
            if (!IsSpawned || !IsOwner) return;

            DLogger.LogDev("Build Mode Enabled", this, LogCategory);

            // A new placement system is made on each enable, so the selected prefab has to be
            // handed to it again below.
            placementSystem = new HexPlacementSystem(this, ghostMaterial, ghostInvalidMaterial);

            InputManager.Instance.RegisterActionCallback(
                new string[] { "Action_Primary", "Action_Secondary" }, OnActionStarted, InputActionPhase.Started);
            InputManager.Instance.RegisterActionCallback(
                new string[] { "Action_Primary", "Action_Secondary" }, OnActionCanceled, InputActionPhase.Canceled);
            InputManager.Instance.RegisterActionCallback(
                new string[] { "Action_Primary", "Action_Secondary" }, OnActionPerformed, InputActionPhase.Performed);
            InputManager.Instance.RegisterActionCallback(
                "Rotate", OnRotate, InputActionPhase.Performed);

            InputManager.Instance.EnableActionMap("BuildMode", true);

            // With nothing selected, the first database entry is chosen and SelectStructure passes
            // it to the new placement system; an empty database leaves nothing selected.
            if (currentStructurePrefab == null && structureDatabase.AllData.Count > 0)
            {
                SelectStructure(structureDatabase.AllData[0].ID);
            }
            else if (currentStructurePrefab != null)
            {
                placementSystem.SetSelectedPrefab(currentStructurePrefab);
            }

            // Attached on every enable and removed in OnDisable.
            netIsValidPlacement.OnValueChanged += OnValidPlacementChanged;
        }

        /// <summary>
        /// Fires when the replicated flag changes, so the ghost follows the server's verdict
        /// between updates as well.
        /// </summary>
        private void OnValidPlacementChanged(bool oldVal, bool newVal) => placementSystem.UpdateGhostMaterial(newVal);

        private void OnDisable()
        {
            if (!IsSpawned || !IsOwner) return;

            DLogger.LogDev("Build Mode Disabled", this, LogCategory);

            placementSystem?.ClearGhost();
            placementSystem?.Clear();
            netIsValidPlacement.OnValueChanged -= OnValidPlacementChanged;

            // The Unity object check skips unregistering when the input manager no longer exists
            // or has been destroyed.
            if (InputManager.Instance)
            {
                InputManager.Instance.UnregisterActionCallback(
                    new string[] { "Action_Primary", "Action_Secondary" }, OnActionStarted, InputActionPhase.Started);
                InputManager.Instance.UnregisterActionCallback(
                    new string[] { "Action_Primary", "Action_Secondary" }, OnActionCanceled, InputActionPhase.Canceled);
                InputManager.Instance.UnregisterActionCallback(
                    new string[] { "Action_Primary", "Action_Secondary" }, OnActionPerformed, InputActionPhase.Performed);
                InputManager.Instance.UnregisterActionCallback(
                    "Rotate", OnRotate, InputActionPhase.Performed);

                InputManager.Instance.EnableActionMap("BuildMode", false);
            }
        }

        /// <summary>
        /// Each update with a hovered tile and a selected structure sends a validation request. The
        /// ghost then shows the value the server last replicated, which can belong to an earlier
        /// tile.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!IsSpawned || !IsOwner) return;

            placementSystem.UpdateHover(targetPlanetSphere);

            if (placementSystem.HoveredTile != null)
            {
                if (currentStructurePrefab != null)
                {
                    RequestPlacementValidationServerRpc(placementSystem.HoveredTile.Data.ID, currentStructureId);
                }

                if (IsOwner)
                {
                    placementSystem.UpdateGhostMaterial(netIsValidPlacement.Value);
                }
            }
        }

        #endregion

        #region Structure Selection

        /// <summary>
        /// An unknown id, or an entry without a prefab, is logged and keeps the previous selection.
        /// On success the id, prefab and data change together and listeners are told.
        /// </summary>
        public void SelectStructure(TileContentID id)
        {
            TileContentData data = structureDatabase.GetStructureByID(id);
            if (data == null || data.Prefab == null)
            {
                DLogger.LogDevError($"Failed to select structure {id}. Data or Prefab missing.", this, LogCategory);
                return;
            }

            currentStructureId = id;
            currentStructurePrefab = data.Prefab;
            CurrentStructureData = data;

            // Null until an owner enable has run; OnEnable then applies the prefab.
            placementSystem?.SetSelectedPrefab(currentStructurePrefab);

            OnStructureSelected?.Invoke(data);
        }

        #endregion

        #region Action Methods

        /// <summary>
        /// Gated on the owner's copy of the server's last verdict; nothing is sent when no
        /// structure is selected.
        /// </summary>
        public void PlaceCurrent(HexTile tile, int rotationIndex)
        {
            if (!IsValidPlacement) return;
            if (currentStructurePrefab == null) return;

            Place(currentStructureId, tile, rotationIndex);
        }

        public void Place(TileContentID id, HexTile tile, int rotationIndex)
        {
            if (id == new TileContentID(TileContentID.INVALID_ID)) return;

            PlaceServerRpc(id, tile.Data.ID, rotationIndex);
        }

        /// <summary>
        /// Server only. The structure must exist, have a prefab, cover every placement cost and fit
        /// on the tile. Example: costs of 3 of A and 2 of B, with 3 A and 1 B held, stop the loop
        /// at B and write false.
        /// </summary>
        private void ValidatePlacement(HexTile tile, TileContentID structureId)
        {
            if (!IsServer) return;

            var data = Database<TileContentDatabase, TileContentID, TileContentData, TileContentDefinition>.Instance.GetStructureByID(structureId);
            var prefab = data?.Prefab;

            if (data == null || prefab == null)
            {
                netIsValidPlacement.Value = false;
                return;
            }

            bool hasResources = true;
            // An empty cost list leaves hasResources true, so a free structure needs only space.
            foreach (var cost in data.PlacementCosts)
            {
                if (!player.PlayerResources.HasResource(cost.itemID, cost.quantity))
                {
                    hasResources = false;
                    break;
                }
            }

            bool hasSpace = tile.CanHoldContent(data.Prefab).ok;
            netIsValidPlacement.Value = hasSpace && hasResources;

        }

        /// <summary>
        /// Prefers the first content, in the tile's order, that is either a structure with the
        /// selected id or a pending proxy. Otherwise it takes the last content. Only structures and
        /// pending proxies lead to a RemoveServerRpc, so other content is never sent.
        /// </summary>
        public void RemoveAt(HexTile tile)
        {
            if (tile == null || !tile.HasContent) return;

            ITileContent contentToRemove = null;

            foreach (var content in tile.AllContents)
            {
                if (content is IStructure s && s.ID == currentStructureId)
                {
                    contentToRemove = content;
                    break;
                }
                if (content is PendingStructureProxy p)
                {
                    contentToRemove = content;
                    break;
                }
            }

            // Fallback used only when the loop found nothing.
            var contents = tile.AllContents.ToArray();
            if (contents.Length > 0 && contentToRemove == null)
            {
                contentToRemove = contents[contents.Length - 1];
            }

            if (contentToRemove is IStructure structure)
            {
                RemoveServerRpc(tile.Data.ID, structure.ID);
            }
            else if (contentToRemove is PendingStructureProxy proxy)
            {
                RemoveServerRpc(tile.Data.ID, proxy.StructureID);
            }
        }

        /// <summary>
        /// Server only. Ratio 1 refunds each placement cost in full and ratio 0 refunds nothing.
        /// </summary>
        private void RefundResources(TileContentData data, float ratio)
        {
            if (!IsServer) return;

            foreach (var stack in data.PlacementCosts)
            {
                // Rounds each cost separately, and Mathf.RoundToInt rounds halves to even, so
                // quantity 5 at ratio 0.5 refunds 2.
                int refundAmount = Mathf.RoundToInt(stack.quantity * ratio);
                player.PlayerResources.AddResource(stack.itemID, refundAmount, out _);
            }
        }

        #endregion

        #region Input Handling

        /// <summary>
        /// These handlers are registered only after OnEnable has created placementSystem on the
        /// owner, so it exists whenever they run.
        /// </summary>
        private void OnActionStarted(InputAction.CallbackContext context)
        {
            placementSystem.OnActionStarted(context);
        }

        private void OnActionCanceled(InputAction.CallbackContext context)
        {
            placementSystem.OnActionCanceled(context);
        }

        private void OnActionPerformed(InputAction.CallbackContext context)
        {
            placementSystem.OnActionPerformed(context);
        }

        private void OnRotate(InputAction.CallbackContext context)
        {
            placementSystem.OnRotate(context);
        }

        #endregion
    }
}
