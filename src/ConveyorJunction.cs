using System;
using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Configurable conveyor junction with rotatable input and output ports.
    /// Derived types define the splitter or merger behaviour through the input/output counts.
    /// </summary>
    public abstract class ConveyorJunction : IOStructure
    {
        // Round-robin positions for filling, emptying and pulling buffers and for pushing to neighbors.
        private int nextBufferToFill;
        private int nextBufferToEmpty;
        private int nextNeighborToPushTo;
        private int nextBufferToPull;

        /// <summary>
        /// Abstract properties to define port counts.
        /// </summary>
        public abstract override int InputTileCount { get; }
        public abstract override int OutputTileCount { get; }

        protected override void OnPlaced(IOPlacementContext ioCtx)
        {
            // A hex tile has six neighbors; ports past that are cut off by the Min clamps in
            // MakePlacementContext.
            if (InputTileCount + OutputTileCount > 6)
            {
                UnityEngine.Debug.LogWarning($"{name}: ConveyorJunction has more than 6 total ports. Some may be ignored.");
            }
            // Only the server keeps the output list, since only the server moves items in Update.
            if(IsServer)
            {
                // Cleared first so placing again does not duplicate outputs.
                outputTiles.Clear();

                foreach(var o in ioCtx.Outputs)
                {
                    outputTiles.Add(o);
                }
            }
        }
        /// <summary>
        /// Calculates the placement context for the junction.
        /// Outputs are placed around the rotation direction and inputs around the opposite direction.
        /// </summary>
        /// <param name="tile">The tile the junction is placed on.</param>
        /// <param name="rotationIndex">The rotation index around the tile's normal.</param>
        /// <returns>An IOPlacementContext with calculated input and output neighbors.</returns>
        public override PlacementContext MakePlacementContext(HexTile tile, int rotationIndex)
        {
            if (tile == null)
                throw new ArgumentNullException(nameof(tile));

            // A tile with no neighbors gets a plain context with no ports.
            if (tile.Neighbors == null || tile.Neighbors.Count == 0)
                return new PlacementContext(tile, GetFootprintTiles(tile), this, 0);

            int count = tile.Neighbors.Count;
            // An out-of-range rotation falls back to the first neighbor instead of throwing.
            if (rotationIndex < 0 || rotationIndex >= count) rotationIndex = 0;

            var outputs = new List<HexTile>();
            var inputs = new List<HexTile>();
            var takenIndices = new HashSet<int>();

            // 1. Calculate Outputs
            // We place these starting from the rotation direction and moving "forward" around the hex.
            int actualOutputs = Mathf.Min(OutputTileCount, count);
            if (actualOutputs > 0)
            {
                // Centers the outputs on the rotation direction; with an even count the extra port
                // falls after it. Example: 3 outputs give offset -1, 1 output gives 0.
                int outStartOffset = -((actualOutputs - 1) / 2); 
                for (int i = 0; i < actualOutputs; i++)
                {
                    // The double modulo keeps the index in range when the offset is negative; C# %
                    // can return a negative value. Example: count 6, rotation 0, three outputs
                    // gives offset -1 and indices 5, 0, 1.
                    int outIdx = (((rotationIndex + outStartOffset + i) % count) + count) % count;
                    outputs.Add(tile.Neighbors[outIdx]);
                    takenIndices.Add(outIdx);
                }
            }

            // 2. Calculate Inputs
            // We place these starting from the direct opposite, skipping indices already taken.
            int remainingCount = count - takenIndices.Count;
            int actualInputs = Mathf.Min(InputTileCount, remainingCount);
            if (actualInputs > 0)
            {
                // Points at the neighbor opposite the rotation direction. Example: count 6,
                // rotation 1 gives index 4.
                int inputBaseIndex = ((rotationIndex + (count / 2)) % count);
                // Centers the inputs on the opposite neighbor the same way the outputs are
                // centered.
                int half = -((actualInputs - 1) / 2);
                int addedInputs = 0;
                // Bounds the scan so it stops even when taken slots block the way; the loop can
                // end with fewer inputs than actualInputs.
                int maxAttempts = actualInputs + takenIndices.Count + 2;

                for (int i = 0; i < maxAttempts && addedInputs < actualInputs; i++)
                {
                    int inIdx = (((inputBaseIndex + half + i) % count) + count) % count;
                    if (!takenIndices.Contains(inIdx))
                    {
                        inputs.Add(tile.Neighbors[inIdx]);
                        takenIndices.Add(inIdx);
                        addedInputs++;
                    }
                }
            }

            return new IOPlacementContext(tile, GetFootprintTiles(tile), this, rotationIndex, outputs, inputs);
        }

        /// <summary>
        /// Attempts to push an item into one of the conveyor junction's input buffers.
        /// Uses round robin logic to distribute items across available buffers.
        /// </summary>
        /// <param name="incomingStack">The item stack to push</param>
        /// <returns>An empty stack if successful, or the original stack if no space was found.</returns>
        public override ItemStack PushItem(ItemStack incomingStack)
        {
            // Nothing to store, so it reports full success.
            if (incomingStack.IsEmpty) return ItemStack.Empty();
            if (netInputBuffers == null || netInputBuffers.Count == 0) return incomingStack;

            int startIndex = nextBufferToFill;

            // Try to fill a buffer starting from our round-robin position
            for (int i = 0; i < netInputBuffers.Count; i++)
            {
                int index = (startIndex + i) % netInputBuffers.Count;
                // Only an empty buffer accepts a stack; stacks are never merged, so a full
                // junction returns the whole stack.
                if (netInputBuffers[index].IsEmpty)
                {
                    netInputBuffers[index] = incomingStack;
                    // Advance round-robin for next time
                    nextBufferToFill = (index + 1) % netInputBuffers.Count;
                    inventoryDirty = true;
                    uiDirty = true;
                    return ItemStack.Empty();
                }
            }

            return incomingStack;
        }
        /// <summary>
        /// Extracts items from one of the conveyor junction's input buffers.
        /// Uses round robin logic to distribute pulls across available buffers.
        /// </summary>
        /// <param name="amount">The desired amount of items to extract.</param>
        /// <returns>An ItemStack containing the extracted items, or an empty stack if no items were available.</returns>
        public ItemStack PullItem(int amount)
        {
            if (amount <= 0 || netInputBuffers == null || netInputBuffers.Count == 0) 
                return ItemStack.Empty();

            int startIndex = nextBufferToPull;

            // Try to pull from a buffer starting from our round-robin position
            for (int i = 0; i < netInputBuffers.Count; i++)
            {
                int index = (startIndex + i) % netInputBuffers.Count;
                ItemStack current = netInputBuffers[index];

                if (!current.IsEmpty)
                {
                    // A partial pull leaves the rest of the stack in the same buffer.
                    int amountToPull = Math.Min(current.quantity, amount);
                    ItemStack extracted = current.WithQuantity(amountToPull);

                    int remaining = current.quantity - amountToPull;
                    netInputBuffers[index] = remaining > 0 ? current.WithQuantity(remaining) : ItemStack.Empty();

                    // Advance round-robin for next time
                    nextBufferToPull = (index + 1) % netInputBuffers.Count;
                    uiDirty = true;
                    return extracted;
                }
            }

            return ItemStack.Empty();
        }

        /// <summary>
        /// Logic for moving items to neighbors.
        /// On the server, tries to push one buffered item to the output tiles.
        /// Uses round robin logic to distribute pushes across available buffers and neighbors.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (!IsServer) return;
            // Without outputs or buffers there is nowhere to move items from or to.
            if (netInputBuffers == null || netInputBuffers.Count == 0 || outputTiles.Count == 0) return;

            int startBuffer = nextBufferToEmpty;
            int bufferIndex = -1;

            // Find a buffer with an item
            for (int i = 0; i < netInputBuffers.Count; i++)
            {
                int index = (startBuffer + i) % netInputBuffers.Count;
                if (!netInputBuffers[index].IsEmpty)
                {
                    bufferIndex = index;
                    break;
                }
            }

            // All buffers are empty, so nothing moves this frame.
            if (bufferIndex == -1) return;

            int startNeighbor = nextNeighborToPushTo;
            ItemStack currentStack = netInputBuffers[bufferIndex];
            bool pushed = false;

            // Try to push the item to each output tile, starting from our round-robin position
            for (int i = 0; i < outputTiles.Count; i++)
            {
                int neighborIndex = (startNeighbor + i) % outputTiles.Count;
                HexTile neighborTile = outputTiles[neighborIndex];

                // 1. Try Item Handlers (Generic inventory)
                if (neighborTile.GetFirstContentOfType<IItemHandler>(out var handler))
                {
                    ItemStack remaining = handler.PushItem(currentStack);
                    // Any accepted quantity counts as progress; the leftover stays in the buffer
                    // for a later frame.
                    if (remaining.quantity < currentStack.quantity)
                    {
                        UpdateBufferAfterPush(bufferIndex, remaining);
                        nextNeighborToPushTo = (neighborIndex + 1) % outputTiles.Count;
                        pushed = true;
                    }
                }
                // 2. Try Procedural Conveyors (Direct mesh transfer)
                else if (neighborTile.GetFirstContentOfType<ProceduralConveyor>(out var conveyor))
                {
                    // A conveyor takes the whole stack or nothing, so the buffer is emptied on
                    // success.
                    if (conveyor.TryAcceptItem(currentStack, transform.position))
                    {
                        UpdateBufferAfterPush(bufferIndex, ItemStack.Empty());
                        nextNeighborToPushTo = (neighborIndex + 1) % outputTiles.Count;
                        pushed = true;
                    }
                }

                if (pushed)
                {
                    // Advance round-robin for buffers
                    nextBufferToEmpty = (bufferIndex + 1) % netInputBuffers.Count;
                    uiDirty = true;
                    break;
                }
            }
        }

        private void UpdateBufferAfterPush(int index, ItemStack remaining)
        {
            netInputBuffers[index] = remaining.IsEmpty ? ItemStack.Empty() : remaining;
        }
    }
}
