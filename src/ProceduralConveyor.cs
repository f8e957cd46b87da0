/*
 * Runs one conveyor belt on a hex tile: the server moves items along it and hands them on, while
 * every peer draws the belt and its items. ConveyorGraphSolver fills the belt's links through
 * ResetFlow, AddInput and SetOutput. The output direction is replicated through two server-written
 * network variables so clients shape the belt the same way. Items live in a replicated list
 * ordered from the front (index 0, nearest the exit) to the back, with progress running from 0 at
 * entry to 1 at the exit. Each frame Update builds the links if needed, simulates on the server,
 * then places the item models by list index.
 */
using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public partial class ProceduralConveyor : Structure
    {
        [Header("Settings")]
        [SerializeField] private float speed = 1f;
        /// <summary>
        /// Used when the item database gives no world model for an item.
        /// </summary>
        [SerializeField] private GameObject fallbackVisualPrefab;
        /// <summary>
        /// Minimum progress gap between neighboring items, in the same 0 to 1 units as progress; a
        /// new item enters only once the last one has moved at least this far.
        /// </summary>
        [SerializeField] private float itemSpacing = 0.35f;
        [SerializeField] private float beltWidth = 0.3f;
        /// <summary>
        /// Lifts the belt quads above the tile plane, and, plus 0.1, sets how high item models
        /// ride.
        /// </summary>
        [SerializeField] private float beltHeight = 0.1f;
        [SerializeField] private Material conveyorMaterial;

        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        /// <summary>
        /// Spawned item models, matched to syncedItems by index and rebuilt wholesale by
        /// RefreshVisualPool.
        /// </summary>
        private readonly List<GameObject> visualPool = new();

        /// <summary>
        /// Whether the belt has an output, and its normalized direction in local space. Only the
        /// server writes these; meshing and item animation read them on every peer.
        /// </summary>
        private readonly NetworkVariable<bool> netHasOutput = new(writePerm: NetworkVariableWritePermission.Server);
        private readonly NetworkVariable<Vector3> netLocalOutputPos = new(writePerm: NetworkVariableWritePermission.Server);
        /// <summary>
        /// Normalized local directions toward input sources. Because this is a set, two sources in
        /// the same direction draw one spur.
        /// </summary>
        private readonly HashSet<Vector3> incomingLocalSources = new();
        /// <summary>
        /// Providers tried on intake in the order they were added; the first to give a non-empty
        /// stack wins that step.
        /// </summary>
        private readonly List<IItemProvider> inputProviders = new();

        // Source of Truth
        private NetworkList<NetworkConveyorItem> syncedItems;

        // Logic State
        private IItemHandler outputHandler;
        /// <summary>
        /// TryPush checks outputHandler before this conveyor target.
        /// </summary>
        private ProceduralConveyor targetConveyor;

        /// <summary>
        /// False until RebuildGraph completes; OnNetworkSpawn clears it so Update rebuilds the
        /// links once after spawning.
        /// </summary>
        private bool graphInitialized = false;

        // Prevents the neighbor-callback feedback loop in Editor/Client
        private static bool IsSolvingInternal = false;

        protected override void Awake()
        {
            base.Awake();
            // Created here so the list exists before OnNetworkSpawn subscribes to it.
            syncedItems = new NetworkList<NetworkConveyorItem>();

            // The belt mesh gets its own child so OnPlaced can hide other renderers without hiding
            // it.
            GameObject meshObj = new GameObject("Conveyor Mesh");
            meshObj.transform.SetParent(transform, false);
            meshFilter = meshObj.AddComponent<MeshFilter>();
            meshRenderer = meshObj.AddComponent<MeshRenderer>();
            meshRenderer.material = conveyorMaterial;

            // Sync material speed with logic speed
            MaterialPropertyBlock block = new();
            meshRenderer.GetPropertyBlock(block);
            // A property block sets _Speed on this renderer alone, leaving the material asset
            // unchanged.
            block.SetFloat("_Speed", speed);
            meshRenderer.SetPropertyBlock(block);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            syncedItems.OnListChanged += OnSyncedItemsChanged;

            // Clients never write the output variables in ResetFlow or SetOutput, so their belt
            // shape comes only from the server's values; each change triggers a fresh solve and
            // redraw.
            if (IsClient && !IsServer)
            {
                // Heal missed direction updates
                netHasOutput.OnValueChanged += (old, newVal) => RebuildGraph();
                netLocalOutputPos.OnValueChanged += (old, newVal) => RebuildGraph();
            }

            // Forces one rebuild on the next Update after spawning.
            graphInitialized = false;
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            if (syncedItems != null) syncedItems.OnListChanged -= OnSyncedItemsChanged;
            // Only the local item models are destroyed; the synced list is left alone.
            ClearVisuals();
        }

        protected override void OnPlaced(PlacementContext ctx)
        {
            base.OnPlaced(ctx);
            RebuildGraph(); // Trigger graph solve with calculated input tiles

            // Deactivates the object of every child renderer other than the generated belt mesh.
            var renderers = GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
            {
                if (r != meshRenderer)
                {
                    r.gameObject.SetActive(false);
                }
            }
        }

        public override void OnNeighborTileChanged(HexTile neighborTile)
        {
            base.OnNeighborTileChanged(neighborTile);
            // A neighbor change re-solves this belt's whole connected patch, not just this belt.
            RebuildGraph();
        }

        private void RebuildGraph()
        {
            // While any conveyor is solving, because the flag is static, nested calls return at
            // once and leave graphInitialized unchanged. With no tile yet it also returns, so
            // Update keeps retrying. Only the belt that runs this method refreshes its item models
            // and sets graphInitialized; other belts reached by the solve only get new links and
            // meshes.
            if (IsSolvingInternal || OriginTile == null) return;

            IsSolvingInternal = true;
            ConveyorGraphSolver.UpdateGraphFrom(this);
            IsSolvingInternal = false;

            // Re-sync visuals (Local only, does not touch NetworkVariables)
            RefreshVisualPool();

            graphInitialized = true;
        }

        private void SpawnVisualForItem(NetworkConveyorItem item)
        {
            var itemData = ItemDatabase.Instance.GetData(item.Stack.itemID);
            // Null item data or a null model falls back to the default prefab; if that is null
            // too, no model is added.
            GameObject prefab = itemData?.WorldModelPrefab ?? fallbackVisualPrefab;

            if (prefab != null)
            {
                visualPool.Add(Instantiate(prefab, transform));
            }
        }

        /// <summary>
        /// Destroys and recreates every item model in list order, so pool index i lines up with
        /// syncedItems[i] again when every item got a model.
        /// </summary>
        private void RefreshVisualPool()
        {
            ClearVisuals();
            foreach (var item in syncedItems)
            {
                SpawnVisualForItem(item);
            }
        }

        protected override void Update()
        {
            base.Update();

            // Safety: If network spawned after tile setup, build graph now
            if (!graphInitialized && OriginTile != null)
            {
                RebuildGraph();
            }

            if (IsServer)
            {
                ServerSimulate();
            }

            // Runs on every peer, the server included.
            UpdateVisualTransforms();
        }

        /// <summary>
        /// One simulation step: at most one item is taken in, every item advances without closing
        /// its spacing gap, and at most one item leaves from the front. Example with speed 1 at 60
        /// frames per second: the step is about 0.0167 progress.
        /// </summary>
        private void ServerSimulate()
        {
            // 1. Try Intake
            if (syncedItems.Count == 0 || syncedItems[^1].Progress >= itemSpacing)
            {
                // Intake is tried only when the belt is empty or its last item has moved at least
                // itemSpacing from the entry.
                foreach (var provider in inputProviders)
                {
                    ItemStack stack = provider.PullItem(1);
                    if (!stack.IsEmpty)
                    {
                        // Item pickup positions are world-space; conveyor reference is in local space
                        Vector3 localEntryPos = transform.InverseTransformPoint(((MonoBehaviour)provider).transform.position);
                        // Normalizing places the entry on a unit-length direction from the belt
                        // center, the same scale as the output position and the mesh spurs.
                        localEntryPos = localEntryPos.normalized;

                        syncedItems.Add(new NetworkConveyorItem
                        {
                            Stack = stack,
                            Progress = 0f,
                            EntryOffset = localEntryPos
                        });
                        break; // Only accept one input per cycle to prevent overcrowding
                    }
                }
            }

            // 2. Move & Queue (Adjacent cannot overlap)
            float moveStep = speed * Time.deltaTime;
            for (int i = 0; i < syncedItems.Count; i++)
            {
                var item = syncedItems[i];
                // The front item is capped at 1.01 so it can reach the 1.0 exit threshold; every
                // other item stops itemSpacing behind the one ahead. Example: with the item ahead
                // at 0.6 and spacing 0.35, this one stops at 0.25.
                float maxNextProgress = (i == 0) ? 1.01f : syncedItems[i - 1].Progress - itemSpacing;

                if (item.Progress < maxNextProgress)
                {
                    item.Progress = Mathf.Min(item.Progress + moveStep, maxNextProgress);
                    // NetworkList holds unmanaged structs, so the edited copy must be written back
                    // for the change to take effect and replicate.
                    syncedItems[i] = item;
                }
            }

            // 3. Try Output
            if (syncedItems.Count > 0 && syncedItems[0].Progress >= 1f)
            {
                // A failed push leaves the front item at the exit, and it holds back every item
                // behind it.
                if (TryPush(syncedItems[0]))
                {
                    syncedItems.RemoveAt(0);
                }
            }
        }

        private bool TryPush(NetworkConveyorItem item)
        {
            // For a handler, success requires an empty remainder. A belt with neither target never
            // pushes, so its items pile up at the exit.
            if (outputHandler != null)
            {
                // Structures (Store/Factory)
                ItemStack remainder = outputHandler.PushItem(item.Stack);
                return remainder.IsEmpty;
            }

            if (targetConveyor != null)
            {
                // Conveyors (Handoff)
                return targetConveyor.TryAcceptItem(item.Stack, transform.position);
            }

            return false;
        }

        public bool TryAcceptItem(ItemStack stack, Vector3 fromWorldPos)
        {
            // Only the server accepts items. The entry check matches provider intake: refuse while
            // the last item is still within itemSpacing of the entry.
            if (!IsServer) return false;

            // Check for physical space at entry
            if (syncedItems.Count > 0 && syncedItems[^1].Progress < itemSpacing)
                return false;

            // Position offsets are kept in the conveyor's local space
            Vector3 localEntryPos = transform.InverseTransformPoint(fromWorldPos);
            localEntryPos = localEntryPos.normalized;

            syncedItems.Add(new NetworkConveyorItem
            {
                Stack = stack,
                Progress = 0f,
                EntryOffset = localEntryPos
            });
            return true;
        }

        private void UpdateVisualTransforms()
        {
            // Each item follows two straight legs: from its entry offset to the center for
            // progress 0 to 0.5, then from the center to the exit for 0.5 to 1. Example: progress
            // 0.75 gives the point halfway between the center and the exit.
            int count = Mathf.Min(visualPool.Count, syncedItems.Count);
            for (int i = 0; i < count; i++)
            {
                var item = syncedItems[i];

                // Use spawn offset so animation starts where item entered
                Vector3 start = item.EntryOffset;
                Vector3 mid = GetConveyorMid();

                // The exit is the replicated output if there is one, else the direction of the
                // facing neighbor, else half a unit along local forward.
                Vector3 end;
                if (netHasOutput.Value)
                {
                    end = netLocalOutputPos.Value;
                }
                else if (OriginTile != null && FacingNeighborIndex >= 0 && FacingNeighborIndex < OriginTile.Neighbors.Count)
                {
                    // Transform the neighbor world position into local space and normalize it
                    Vector3 worldNeighborPos = OriginTile.Neighbors[FacingNeighborIndex].WorldPosition;
                    end = transform.InverseTransformPoint(worldNeighborPos).normalized;
                }
                else
                {
                    end = Vector3.forward * 0.5f;
                }

                Vector3 currentPos = (item.Progress <= 0.5f) ? Vector3.Lerp(start, mid, item.Progress * 2f) : Vector3.Lerp(mid, end, (item.Progress - 0.5f) * 2f);

                visualPool[i].transform.localPosition = currentPos + (Vector3.up * (beltHeight + 0.1f));

                Vector3 moveDir = (item.Progress < 0.5f) ? (mid - start) : (end - mid);
                // Rotation is skipped when a leg is nearly zero length, since it gives
                // LookRotation no direction.
                if (moveDir.sqrMagnitude > 0.001f)
                    visualPool[i].transform.localRotation = Quaternion.LookRotation(moveDir, Vector3.up);
            }
        }

        private void ClearVisuals()
        {
            foreach (var go in visualPool) if (go != null) Destroy(go);
            visualPool.Clear();
        }

        /// <summary>
        /// Only the server resets the replicated output; on clients those values stay as last
        /// received.
        /// </summary>
        public void ResetFlow()
        {
            incomingLocalSources.Clear();
            inputProviders.Clear();
            outputHandler = null;
            targetConveyor = null;
            if (IsServer)
            {
                netHasOutput.Value = false;
                netLocalOutputPos.Value = Vector3.zero;
            }
        }

        public void AddInput(Vector3 worldSrc, IItemProvider p = null)
        {
            var localSrc = transform.InverseTransformPoint(worldSrc).normalized;
            // Equal directions collapse in the set, and each provider is kept only once.
            incomingLocalSources.Add(localSrc);

            if (p != null && !inputProviders.Contains(p))
                inputProviders.Add(p);
        }

        /// <summary>
        /// Both targets are overwritten, so a call with only a handler clears any earlier target
        /// conveyor, and a call with only a conveyor clears any earlier handler.
        /// </summary>
        public void SetOutput(Vector3 worldDst, IItemHandler h = null, ProceduralConveyor c = null)
        {
            if (IsServer)
            {
                netHasOutput.Value = true;
                Vector3 localDst = transform.InverseTransformPoint(worldDst);
                netLocalOutputPos.Value = localDst.normalized;
            }
            outputHandler = h;
            targetConveyor = c;
        }

        public IEnumerable<ProceduralConveyor> GetNeighborConveyors()
        {
            // Returns every conveyor on any neighbor tile, whichever way either faces, which lets
            // the solver's search cover a whole connected patch.
            return OriginTile.Neighbors.SelectMany(t => t.GetContentsOfType<ProceduralConveyor>());
        }

        /// <summary>
        /// Builds the belt as flat quads: one from each input direction to the center, plus one
        /// from the center to the exit. It reads the replicated output values, so on clients the
        /// shape follows the server.
        /// </summary>
        public void GenerateMesh()
        {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            List<Vector2> uvs = new List<Vector2>();

            bool hasOutput = netHasOutput.Value;
            Vector3 outPos = netLocalOutputPos.Value;
            Vector3 mid = GetConveyorMid();

            // Scenario 1: Isolated or Direction-less (Fallback to straight belt)
            if (incomingLocalSources.Count == 0 && !hasOutput)
            {
                // With no inputs and no output, the belt becomes one straight quad through the
                // center, running from the side opposite the facing direction to the facing
                // direction.
                Vector3 target = Vector3.forward * 0.5f;

                if (OriginTile != null && FacingNeighborIndex >= 0 && FacingNeighborIndex < OriginTile.Neighbors.Count)
                {
                    // Point the belt toward the facing neighbor
                    target = transform.InverseTransformPoint(OriginTile.Neighbors[FacingNeighborIndex].WorldPosition).normalized;
                }

                AddBox(-target, target, verts, tris, uvs);
            }
            // Scenario 2: Standard L-Shape Logic
            else
            {
                // 1. All incoming sources converge at the middle pivot
                foreach (var localSrc in incomingLocalSources)
                {
                    AddBox(localSrc, mid, verts, tris, uvs);
                }

                // 2. Middle pivot goes to ANY valid output offset
                if (hasOutput)
                {
                    AddBox(mid, outPos, verts, tris, uvs);
                }
                else
                {
                    // Sink belt: just push it out flat to reach the tile edge if free-running
                    AddBox(mid, Vector3.forward, verts, tris, uvs);
                }
            }

            // The belt mesh built last time is this component's own; it goes before the new one.
            Destroy(meshFilter.mesh);
            meshFilter.mesh = new Mesh
            {
                vertices = verts.ToArray(),
                triangles = tris.ToArray(),
                uv = uvs.ToArray()
            };
            meshFilter.mesh.RecalculateNormals();
        }

        /// <summary>
        /// The pivot is the local origin, shared by the mesh and the item animation.
        /// </summary>
        private Vector3 GetConveyorMid()
        {
            // Keep the mesh extruded above the base tile plane while the center stays on the hex tile.
            return Vector3.zero;
        }

        /// <summary>
        /// Adds one flat quad at beltHeight, beltWidth wide, from start to end; it has no sides or
        /// bottom. Segments with a squared length under 0.001 (about 0.03 units) are skipped. V
        /// runs from the segment length at start to 0 at end, so the texture repeats once per unit.
        /// </summary>
        private void AddBox(Vector3 start, Vector3 end, List<Vector3> verts, List<int> tris, List<Vector2> uvs)
        {
            if ((start - end).sqrMagnitude < 0.001f) return;

            Vector3 forward = (end - start).normalized;
            Vector3 side = Vector3.Cross(Vector3.up, forward).normalized * (beltWidth * 0.5f);
            int v = verts.Count;

            verts.Add(start - side + Vector3.up * beltHeight);
            verts.Add(start + side + Vector3.up * beltHeight);
            verts.Add(end - side + Vector3.up * beltHeight);
            verts.Add(end + side + Vector3.up * beltHeight);

            // Two triangles, (0,2,3) and (0,3,1), cover the quad; their winding decides which face
            // is the front.
            tris.AddRange(new[] { v, v + 2, v + 3, v, v + 3, v + 1 });

            float dist = (end - start).magnitude;
            uvs.Add(new Vector2(0, dist));
            uvs.Add(new Vector2(1, dist));
            uvs.Add(new Vector2(0, 0));
            uvs.Add(new Vector2(1, 0));
        }
    }
}
