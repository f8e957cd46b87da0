/*
 * Structure with a fixed number of lifts that carry pushed items up into the owning player's
 * resources. PushItem fills per-lift buffer slots, limited by stack size and by the storage room
 * the player has left. On the server, Update moves a filled slot onto an idle lift at most once
 * per processingInterval. It then raises the lift over processingTime, adds the load to
 * PlayerResources at the top, and lowers the lift again before it goes idle. Lift heights go into
 * a NetworkList that each peer eases its visuals toward.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common.Attributes;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class SpaceElevator : IOStructure, IItemHandler
    {
        [Header("Visual")]
        [SerializeField][InfoBox("Should match Processing Buffer Size for proper visuals")] private GameObject[] elevatorVisuals;

        /// <summary>
        /// Sets the length of every per-lift array in Awake, and also the input tile count.
        /// </summary>
        [SerializeField] private int processingBufferSize = 3;
        [SerializeField] private float processingInterval = 1f;
        [SerializeField] private float processingTime = 5f;
        [SerializeField] private Vector2 elevatorVisualHeightRange = new(1.6f, 25.6f);

        /// <summary>
        /// Target height per lift; the server fills it at the bottom on spawn and rewrites an entry
        /// each frame while that lift moves.
        /// </summary>
        private readonly NetworkList<float> netVisualHeights = new();
        /// <summary>
        /// Parallel per-lift arrays indexed by lift: items waiting, items riding, time spent in the
        /// current move, and the move state.
        /// </summary>
        private ItemStack[] processingBuffer;
        private ItemStack[] activeProcessing;
        private float[] processingProgress;
        private ProcessingState[] processingStates;
        private float processingTimer;

        /// <summary>
        /// Set in OnPlaced from the owner of the tile's planet; PushItem and delivery at the top
        /// both use it, so the structure must be placed first.
        /// </summary>
        private PlayerResources playerResources;

        public override int InputTileCount => processingBufferSize;
        public override int OutputTileCount => 0;
        public override int FootprintSize => 1;

        protected override void Awake()
        {
            base.Awake();

            processingBuffer = new ItemStack[processingBufferSize];
            activeProcessing = new ItemStack[processingBufferSize];
            processingProgress = new float[processingBufferSize];
            processingStates = new ProcessingState[processingBufferSize];
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (IsServer)
            {
                for (int i = 0; i < processingBufferSize; i++)
                    netVisualHeights.Add(elevatorVisualHeightRange.x);
            }

            // Clients move their visuals whenever the list changes; the server also applies
            // heights in every Update.
            if (netVisualHeights != null)
                netVisualHeights.OnListChanged += (_) => ApplyVisualHeights();
        }

        protected override void OnPlaced(IOPlacementContext ctx)
        {
            base.OnPlaced(ctx);

            playerResources = ctx.Tile.Planet.Owner.PlayerResources;
        }

        public override ItemStack PushItem(ItemStack incomingStack)
        {
            if (incomingStack.IsEmpty) return incomingStack;

            ItemData incomingItemData = ZenleVia.PlanetFactory.Databases.Database<ItemDatabase, ItemID, ItemData, ItemDefinition>.Instance.GetData(incomingStack.itemID);

            if (incomingItemData == null)
                return incomingStack;

            if (!HasAcceptedCategory(incomingItemData))
                return incomingStack;

            // Quick reject when not even one more unit of this item fits.
            if (!playerResources.CanFitResource(incomingStack.itemID, 1))
                return incomingStack;

            // What the buffer and the lifts already hold of this item will need storage room too;
            // each transfer below adds to it.
            int pending = 0;
            for (int k = 0; k < processingBuffer.Length; k++)
            {
                if (processingBuffer[k].itemID == incomingStack.itemID) pending += processingBuffer[k].quantity;
                if (activeProcessing[k].itemID == incomingStack.itemID) pending += activeProcessing[k].quantity;
            }

            for (int i = 0; i < processingBuffer.Length; i++)
            {
                ref ItemStack slot = ref processingBuffer[i];

                // Slots holding another item are skipped, so one push can spread over several
                // slots.
                if (!slot.IsEmpty && slot.itemID != incomingStack.itemID)
                    continue;

                // An empty slot offers a full stack; a slot already holding this item offers what
                // is left up to MaxStackSize.
                int spaceInSlot = slot.IsEmpty ? incomingItemData.MaxStackSize : Mathf.Max(0, incomingItemData.MaxStackSize - slot.quantity);

                int spaceInStorage = 0;
                // Finds the largest amount that still fits together with pending: with 4 pending
                // and 5 incoming it tests totals 9, 8, 7, 6, 5, and if 7 is the first to fit,
                // spaceInStorage is 3.
                for (int j = incomingStack.quantity; j > 0; j--)
                {
                    if (playerResources.CanFitResource(incomingStack.itemID, j + pending))
                    {
                        spaceInStorage = j;
                        break;
                    }
                }

                // E.g. MaxStackSize 50 with 45 in the slot, 10 incoming and storage room for 8
                // moves 5, and the remaining 5 go on to the next slot.
                int toTransfer = Mathf.Min(spaceInSlot, incomingStack.quantity, spaceInStorage);

                if (toTransfer > 0)
                {
                    slot = slot.IsEmpty ? new ItemStack(incomingStack.itemID, toTransfer) : new ItemStack(slot.itemID, slot.quantity + toTransfer);

                    incomingStack.quantity -= toTransfer;
                    pending += toTransfer;

                    if (incomingStack.quantity <= 0)
                        return ItemStack.Empty();
                }
            }

            // Whatever the slots or storage could not take goes back to the caller.
            return incomingStack;
        }

        protected override void Update()
        {
            base.Update();

            if (!IsServer) return;

            TryStartProcessing();
            UpdateProcessing();
            ApplyVisualHeights();
        }

        private void TryStartProcessing()
        {
            processingTimer += Time.deltaTime;
            // Lifts launch in batches once per interval, so a slot filled just after a launch
            // waits up to processingInterval.
            if (processingTimer < processingInterval) return;

            processingTimer = 0f;

            for (int i = 0; i < processingBuffer.Length; i++)
            {
                // A lift takes the whole slot only when it is idle at the bottom, which frees the
                // slot for PushItem again.
                if (!processingBuffer[i].IsEmpty && processingStates[i] == ProcessingState.Idle)
                {
                    activeProcessing[i] = processingBuffer[i];
                    processingBuffer[i] = ItemStack.Empty();
                    processingProgress[i] = 0f;
                    processingStates[i] = ProcessingState.GoingUp;
                }
            }
        }

        private void UpdateProcessing()
        {
            for (int i = 0; i < activeProcessing.Length; i++)
            {
                if (processingStates[i] == ProcessingState.Idle) continue;

                processingProgress[i] += Time.deltaTime;
                // SmoothStep eases the move: with processingTime 5, 2.5 seconds in gives t 0.5,
                // halfway between the two heights.
                float t = Mathf.Clamp01(processingProgress[i] / processingTime);
                t = Mathf.SmoothStep(0f, 1f, t);

                float height = elevatorVisualHeightRange.x;

                if (processingStates[i] == ProcessingState.GoingUp)
                {
                    height = Mathf.Lerp(elevatorVisualHeightRange.x, elevatorVisualHeightRange.y, t);

                    // Progress keeps rising at the top, so delivery is tried again each frame
                    // until the load is gone.
                    if (processingProgress[i] >= processingTime)
                    {
                        int notAdded = 0;
                        // The out value is pushed back into the buffer when positive; what the
                        // buffer does not take either stays on the lift, which waits at the top
                        // and tries again next frame.
                        if (playerResources.AddResource(activeProcessing[i].itemID, activeProcessing[i].quantity, out notAdded))
                        {
                            if (notAdded > 0)
                                notAdded = PushItem(new ItemStack(activeProcessing[i].itemID, notAdded)).quantity;
                        }

                        if (notAdded > 0)
                        {
                            activeProcessing[i].quantity = notAdded;
                        }
                        else
                        {
                            // Only a fully delivered load resets progress and starts the descent.
                            activeProcessing[i] = ItemStack.Empty();
                            processingProgress[i] = 0f;
                            processingStates[i] = ProcessingState.GoingDown;
                        }
                    }
                }
                else if (processingStates[i] == ProcessingState.GoingDown)
                {
                    // The descent also takes processingTime, so one cycle lasts at least twice
                    // processingTime, plus any wait at the top or for the next launch.
                    height = Mathf.Lerp(elevatorVisualHeightRange.y, elevatorVisualHeightRange.x, t);

                    if (processingProgress[i] >= processingTime)
                    {
                        processingProgress[i] = 0f;
                        processingStates[i] = ProcessingState.Idle;
                    }
                }

                // Only moving lifts write here; an idle lift's entry keeps the last value written,
                // which is the bottom after a descent.
                if (IsServer && netVisualHeights != null && i < netVisualHeights.Count)
                    netVisualHeights[i] = height;
            }
        }

        private void ApplyVisualHeights()
        {
            if (netVisualHeights == null) return;

            for (int i = 0; i < netVisualHeights.Count; i++)
            {
                if (i >= elevatorVisuals.Length || elevatorVisuals[i] == null) continue;

                Vector3 pos = elevatorVisuals[i].transform.localPosition;
                // Each call covers a fifth of the remaining distance, so the visual eases toward
                // its target rather than snapping: from 0 toward 10 it goes to 2, then 3.6.
                pos.y = Mathf.Lerp(pos.y, netVisualHeights[i], 0.2f);
                elevatorVisuals[i].transform.localPosition = pos;
            }
        }

        /// <summary>
        /// Only an Idle lift takes a new load; GoingUp and GoingDown each last processingTime.
        /// </summary>
        private enum ProcessingState { Idle, GoingUp, GoingDown }
    }
}
