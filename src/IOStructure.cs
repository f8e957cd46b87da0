using System;
using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZenleVia.PlanetFactory {

  /// <summary>
  /// Base class for structures with input and output buffers.
  /// </summary>
  public abstract class IOStructure : Structure, IItemHandler, IItemProvider, IConveyorConnectable {
    [Header("IO Settings")]
    [SerializeField]
    protected ItemCategories acceptedItemCategories;

    [Header("Connection Ports")]
    [SerializeField]
    private ConnectionPort connectionPortPrefab;

    [SerializeField]
    private float conveyorConnectDistance = 0.5f; // Distance around structure to connect conveyors

    #region IO Tiles
    /// <summary>
    /// Number of input tiles the structure can accept.
    /// A structure will attempt to allocate this many tiles to its inputs, but may have fewer if not enough neighbors are available.
    /// </summary>
    public abstract int InputTileCount { get; }
    /// <summary>
    /// Number of output tiles the structure can have.
    /// A structure will attempt to allocate this many tiles to its outputs.
    /// </summary>
    public virtual int OutputTileCount => 1;
    public float ConveyorConnectDistance => conveyorConnectDistance;
    protected readonly List<HexTile> inputTiles = new();
    /// <summary>
    /// Read-only access to the list of input tiles.
    /// </summary>
    public IReadOnlyList<HexTile> InputTiles => inputTiles.AsReadOnly();
    protected readonly List<HexTile> outputTiles = new();
    /// <summary>
    /// Read-only access to the list of output tiles.
    /// </summary>
    public IReadOnlyList<HexTile> OutputTiles => outputTiles.AsReadOnly();
    /// <summary>
    /// List of Tile IDs used for network synchronization.
    /// </summary>
    protected NetworkList<int> netInputTileIDs = new();
    protected NetworkList<int> netOutputTileIDs = new();
    #endregion

    #region Buffers
    protected NetworkList<ItemStack> netInputBuffers;
    protected bool inventoryDirty = false;
    /// <summary>
    /// Single output buffer shared by all outputs.
    /// </summary>
    protected NetworkVariable<ItemStack> netOutputBuffer = new(ItemStack.Empty());
    #endregion

    /// <summary>
    /// Flag indicating whether the UI needs to be updated due to changes in buffers or state.
    /// </summary>
    protected bool uiDirty = false;
    /// <summary>
    /// Example status display for demonstration purposes.
    /// </summary>
    protected TextMeshPro statusDisplay;

    protected override void Awake() {
      base.Awake();
      // The network containers are created in Awake, before spawning, so Netcode can register them
      // with the object.
      netInputBuffers = new(); // Default to no inputs until placed
      netOutputBuffer = new(ItemStack.Empty()); // Default to no output until placed
    }

    public override void OnNetworkSpawn() {
      base.OnNetworkSpawn();
      netOutputBuffer.OnValueChanged += (_, _) => {
        uiDirty = true;
      };
    }

    /// <summary>
    /// Rebuilds the input and output tile lists from the synchronized tile IDs.
    /// </summary>
    protected override void ReconstructLateJoin() {
      base.ReconstructLateJoin();

      // Validate against the synchronized tile counts
      if (netInputTileIDs.Count != inputTiles.Count || netOutputTileIDs.Count != outputTiles.Count) {
        // When the synchronized ID counts differ from the current tile lists, the lists are left
        // untouched.
        Debug.LogWarning($"Late join reconstruction mismatch for {ID}. Expected {inputTiles.Count} input tiles and {outputTiles.Count} output tiles, but got {netInputTileIDs.Count} and {netOutputTileIDs.Count}.");
        return;
      }

      // Clear any existing tiles that might have been set incorrectly
      inputTiles.Clear();
      outputTiles.Clear();

      // Reconstruct from synchronized IDs
      NetworkPlanet planet = OriginTile.Planet;
      if (planet == null) {
        Debug.LogError($"Parent tile's planet is null during late join reconstruction for {ID}.");
        return;
      }

      // IDs that cannot be resolved are skipped with a warning, so the lists can end up shorter
      // than the synchronized ID lists.
      foreach (int id in netInputTileIDs) {
        HexTile tile = planet.HexSphere.GetTile(id);
        if (tile != null) {
          inputTiles.Add(tile);
        } else {
          Debug.LogWarning($"Could not find input tile with ID {id} during late join reconstruction for {ID}.");
        }
      }

      foreach (int id in netOutputTileIDs) {
        HexTile tile = planet.HexSphere.GetTile(id);
        if (tile != null) {
          outputTiles.Add(tile);
        } else {
          Debug.LogWarning($"Could not find output tile with ID {id} during late join reconstruction for {ID}.");
        }
      }
    }

    #region Item Handling
    /// <summary>
    /// Pulls items from the output buffer.
    /// </summary>
    /// <remarks>
    /// Answer to the server. Even though clients can access this method, it will have no effect.
    /// </remarks>
    public ItemStack PullItem(int amount) {
      // An unspawned structure reports nothing available instead of touching network state.
      if (!IsSpawned) { return ItemStack.Empty(); }
      if (netOutputBuffer.Value.quantity <= 0) { return ItemStack.Empty(); }

      // This never pulls more than is buffered. Asking for 8 with 5 held returns 5 and empties the
      // buffer.
      int amountToPull = Mathf.Min(amount, netOutputBuffer.Value.quantity);
      ItemStack pulled = new(netOutputBuffer.Value.itemID, amountToPull);

      ItemStack buffer = netOutputBuffer.Value;
      buffer.quantity -= amountToPull;
      // Resetting to ItemID.None lets AddToOutput accept a different item afterwards.
      if (buffer.quantity == 0) {
        buffer.itemID = ItemID.None;
      }
      // ItemStack is a value type held by a NetworkVariable, so the modified copy must be assigned
      // back for the change to apply and sync.
      netOutputBuffer.Value = buffer;

      uiDirty = true;
      return pulled;
    }

    /// <summary>
    /// Attempts to push an item into the input buffer. Returns any leftover items that couldn't be accepted.
    /// </summary>
    /// <remarks>
    /// Answer to the server. Even though clients can access this method, it will have no effect.
    /// </remarks>
    public virtual ItemStack PushItem(ItemStack incomingStack) {
      if (!IsSpawned) { return incomingStack; }

      // Check if we have input buffers
      if (netInputBuffers == null || netInputBuffers.Count == 0) { return incomingStack; }
      if (incomingStack.quantity <= 0) { return incomingStack; }

      // Check if this structure accepts this item category
      ItemData itemData = ItemDatabase.Instance.GetData(incomingStack.itemID);
      if (itemData == null || !HasAcceptedCategory(itemData) || !CanAcceptItem(itemData)) { return incomingStack; }

      int maxStackSize = itemData.MaxStackSize;
      int targetBufferIndex = -1;

      // First, try to find a buffer that already contains this item
      for (int i = 0; i < netInputBuffers.Count; i++) {
        if (netInputBuffers[i].itemID == incomingStack.itemID) {
          targetBufferIndex = i;
          break;
        }
      }

      // If no existing buffer found, find an empty one
      if (targetBufferIndex == -1) {
        for (int i = 0; i < netInputBuffers.Count; i++) {
          if (netInputBuffers[i].itemID == ItemID.None) {
            targetBufferIndex = i;
            break;
          }
        }
      }

      // If we still don't have a target buffer, we can't accept this item
      if (targetBufferIndex == -1) { return incomingStack; }

      // Add items to the target buffer
      ItemStack buffer = netInputBuffers[targetBufferIndex];
      // Adds only up to the item's max stack size. With a limit of 100, 90 already held and 25
      // incoming, 10 are added and a stack of 15 is returned. A matching buffer that is already
      // full adds nothing, and the whole stack comes back.
      int amountToAdd = Mathf.Min(maxStackSize - buffer.quantity, incomingStack.quantity);

      if (amountToAdd > 0) {
        if (buffer.itemID == ItemID.None) {
          // Empty buffer, set the item type and quantity
          netInputBuffers[targetBufferIndex] = new ItemStack(incomingStack.itemID, amountToAdd);
        } else {
          // Existing buffer, just add to the quantity
          buffer.quantity += amountToAdd;
          netInputBuffers[targetBufferIndex] = buffer;
        }

        // Subtract the added amount from the incoming stack
        incomingStack.quantity -= amountToAdd;
        inventoryDirty = true;
        uiDirty = true;
      }

      // Return any leftover items that couldn't be accepted
      return incomingStack;
    }

    protected bool HasAcceptedCategory(ItemData itemData) {
      // This is a flag intersection: one shared category is enough, and an empty
      // acceptedItemCategories rejects everything.
      return (itemData.Categories & acceptedItemCategories) != 0;
    }

    /// <summary>
    /// Subclasses can refuse an item here after the category check has passed.
    /// </summary>
    protected virtual bool CanAcceptItem(ItemData itemData) { return true; }
    #endregion

    #region Placement + Tiles
    /// <summary>
    /// Called when this structure is placed onto a tile.
    /// Sets up any required input and output tiles.
    /// </summary>
    protected sealed override void OnPlaced(PlacementContext ctx) {
      base.OnPlaced(ctx);

      // Only IOPlacementContext carries inputs and outputs; any other context type throws.
      if (ctx is not IOPlacementContext ioCtx) {
        throw new ArgumentException("PlacementContext must be of type IOPlacementContext", nameof(ctx));
      }

      outputTiles.Clear();
      if (OutputTileCount > 0 && ioCtx.PrimaryOutput != null) {
        outputTiles.Add(ioCtx.PrimaryOutput);
      }

      inputTiles.Clear();
      inputTiles.AddRange(ioCtx.Inputs);

      // The tile lists are built on every peer, but the synchronized IDs and buffers are written
      // only by the server.
      if (IsServer) {
        netOutputTileIDs.Clear();
        foreach (HexTile outputTile in outputTiles) {
          netOutputTileIDs.Add(outputTile.Data.ID);
        }
        netInputTileIDs.Clear();
        foreach (HexTile inputTile in inputTiles) {
          netInputTileIDs.Add(inputTile.Data.ID);
        }

        // Initialize input buffers for each input tile
        netInputBuffers.Clear();
        // There is one input buffer per input tile, in the same order as inputTiles.
        for (int i = 0; i < inputTiles.Count; i++) {
          netInputBuffers.Add(ItemStack.Empty());
        }
        netOutputBuffer.Value = ItemStack.Empty(); // Initialize with empty stack.
      }

      SetupStatusDisplay(); // Example method to set up UI.
      inventoryDirty = true;
      uiDirty = true;

      SpawnConnectionPorts();

      // This runs last, so subclass overrides see the tiles, buffers and ports already set up.
      OnPlaced(ioCtx); // Extension point
    }

    /// <summary>
    /// Called when this structure is placed onto a tile.
    /// Sets up any required input and output tiles.
    /// </summary>
    protected virtual void OnPlaced(IOPlacementContext ctx) { }

    protected override PlacementContext ReconstructPlacementContextClient() {
      List<HexTile> inputs = new();
      // IDs are resolved in the server's order, so input indices line up with the server's input
      // buffers.
      foreach (int id in netInputTileIDs) {
        inputs.Add(OriginTile.Planet.HexSphere.GetTile(id));
      }
      List<HexTile> outputs = new();
      foreach (int id in netOutputTileIDs) {
        outputs.Add(OriginTile.Planet.HexSphere.GetTile(id));
      }

      return new IOPlacementContext(
          OriginTile,
          GetFootprintTiles(OriginTile),
          this,
          netFacingNeighborIndex.Value,
          outputs,
          inputs
      );
    }
    #endregion

    /// <summary>
    /// Creates a PlacementContext for this structure at the specified tile and rotation.
    /// This is mainly used for query purposes.
    /// </summary>
    public override PlacementContext MakePlacementContext(HexTile tile, int rotationIndex) {
      if (tile == null) {
        throw new ArgumentNullException(nameof(tile));
      }

      int neighborCount = tile.Neighbors.Count;
      // Neighbor counts vary per tile, so the index is clamped to this tile's range.
      rotationIndex = Mathf.Clamp(rotationIndex, 0, neighborCount - 1);

      // Allocate output tiles
      List<HexTile> outputs = new();
      // we only need to consider ONE output tile for now
      bool hasOutput = OutputTileCount > 0;
      if (hasOutput) {
        // Only one output tile is allocated, whatever OutputTileCount is, matching the single
        // shared output buffer.
        outputs.Add(TileHelpers.GetTileAtDepth(tile, rotationIndex, FootprintSize + 1));
      }

      // Allocate input tiles
      List<HexTile> inputs = new();
      // The output direction is reserved, so a 6-neighbor tile offers at most 5 inputs even if
      // InputTileCount is higher.
      int inputsToAllocate = Mathf.Min(InputTileCount, neighborCount - (hasOutput ? 1 : 0));

      if (inputsToAllocate > 0) {
        // Try to place inputs on sides perpendicular to output
        int sideDepth = FootprintSize + 1;

        if (hasOutput) {
          // This is the side opposite the output. With 6 neighbors and the output at index 1, the
          // base is (1 + 3) % 6 = 4, so two inputs land on 3 and 5.
          int inputBaseIndex = (rotationIndex + (neighborCount / 2)) % neighborCount;

          // Distribute inputs symmetrically around the opposite side
          if (inputsToAllocate == 1) {
            inputs.Add(TileHelpers.GetTileAtDepth(tile, inputBaseIndex, sideDepth));
          } else if (inputsToAllocate == 2) {
            inputs.Add(TileHelpers.GetTileAtDepth(tile, (inputBaseIndex - 1 + neighborCount) % neighborCount, sideDepth));
            inputs.Add(TileHelpers.GetTileAtDepth(tile, (inputBaseIndex + 1) % neighborCount, sideDepth));
          } else if (inputsToAllocate == 3) {
            inputs.Add(TileHelpers.GetTileAtDepth(tile, (inputBaseIndex - 1 + neighborCount) % neighborCount, sideDepth));
            inputs.Add(TileHelpers.GetTileAtDepth(tile, inputBaseIndex, sideDepth));
            inputs.Add(TileHelpers.GetTileAtDepth(tile, (inputBaseIndex + 1) % neighborCount, sideDepth));
          } else {
            // For 4+, spread evenly across available sides
            List<int> availableIndices = new();
            for (int i = 0; i < neighborCount; i++) {
              if (i != rotationIndex) { // Skip output direction
                availableIndices.Add(i);
              }
            }
            // Sample evenly across available sides
            for (int i = 0; i < inputsToAllocate; i++) {
              // inputsToAllocate is at least 4 here, so the divisor is never zero. With 6
              // neighbors and the output at 0, the free sides are 1 to 5, and four inputs take
              // list positions 0, 1, 3 and 4, which are sides 1, 2, 4 and 5.
              float t = (float)i / (inputsToAllocate - 1);
              int sampleIndex = Mathf.RoundToInt(Mathf.Lerp(0, availableIndices.Count - 1, t));
              inputs.Add(TileHelpers.GetTileAtDepth(tile, availableIndices[sampleIndex], sideDepth));
            }
          }
        } else {
          // No output (sink), just distribute evenly
          for (int i = 0; i < inputsToAllocate; i++) {
            // Without an output, the first input faces the rotation direction. With 6 neighbors
            // and 3 inputs the step is 2, giving indices r, r + 2 and r + 4.
            float step = (float)neighborCount / inputsToAllocate;
            int neighborIndex = (rotationIndex + Mathf.RoundToInt(i * step)) % neighborCount;
            inputs.Add(TileHelpers.GetTileAtDepth(tile, neighborIndex, sideDepth));
          }
        }
      }

      return new IOPlacementContext(
          tile,
          GetFootprintTiles(tile),
          this,
          rotationIndex,
          outputs,
          inputs
      );
    }

    /// <summary>
    /// Adds items to the output buffer, respecting max stack size.
    /// Skips if different item type is already present.
    /// </summary>
    protected void AddToOutput(ItemStack output) {
      ItemStack buffer = netOutputBuffer.Value;
      if (buffer.itemID == ItemID.None) {
        buffer = output;
      } else if (buffer.itemID == output.itemID) {
        buffer.quantity += output.quantity;
      } else {
        return; // Incompatible type, skip until buffer is cleared
      }

      // Items with no database entry fall back to a cap of 999. Anything above the cap is dropped
      // rather than returned: 95 held plus 10 with a cap of 100 leaves 100.
      int maxStack = ItemDatabase.Instance.GetData(buffer.itemID)?.MaxStackSize ?? 999;
      buffer.quantity = Mathf.Min(buffer.quantity, maxStack);
      netOutputBuffer.Value = buffer;
    }

    /// <summary>
    /// Consumes items from any input buffer that matches the specified item ID.
    /// Returns true if successful, false otherwise.
    /// </summary>
    protected bool ConsumeFromInput(ItemID itemId, int amount) {
      int remaining = amount;

      for (int i = 0; i < netInputBuffers.Count; i++) {
        ItemStack buffer = netInputBuffers[i];

        if (buffer.itemID != itemId) { continue; }

        // Buffers are drained in index order. Buffers emptied before a shortfall stay emptied when
        // this returns false, so checking HasInputQuantity first avoids a partial consume.
        if (buffer.quantity >= remaining) {
          buffer.quantity -= remaining;
          if (buffer.quantity == 0) { buffer.itemID = ItemID.None; }
          netInputBuffers[i] = buffer; // Write back modified stack
          return true;
        } else {
          remaining -= buffer.quantity;
          buffer.quantity = 0;
          buffer.itemID = ItemID.None;
          netInputBuffers[i] = buffer; // Write back modified stack
        }
      }

      return false;
    }

    /// <summary>
    /// Consume from a specific input buffer if it contains enough of the specified item.
    /// </summary>
    protected bool ConsumeFromInput(int inputIndex, int amount) {
      if (netInputBuffers == null || inputIndex < 0 || inputIndex >= netInputBuffers.Count) {
        return false;
      }

      ItemStack buffer = netInputBuffers[inputIndex];
      // This succeeds only when this one buffer holds enough; otherwise nothing changes.
      if (buffer.quantity >= amount) {
        buffer.quantity -= amount;
        if (buffer.quantity == 0) { buffer.itemID = ItemID.None; }
        netInputBuffers[inputIndex] = buffer;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Checks if any input buffer contains the specified quantity of an item.
    /// </summary>
    protected bool HasInputQuantity(ItemID itemId, int amount) {
      int total = 0;

      // The total is summed across every buffer holding the item, so 3 and 4 in two buffers
      // satisfy an amount of 7.
      foreach (ItemStack stack in netInputBuffers) {
        if (stack.itemID == itemId) {
          total += stack.quantity;
        }
      }

      return total >= amount;
    }

    /// <summary>
    /// Internal function to set up the status display text beneath the structure.
    /// </summary>
    protected virtual void SetupStatusDisplay() {
      statusDisplay = TextMeshUtils.CreateWorldText(
          "Status: ",
          transform,
          Vector3.up * 2.5f,
          1,
          Color.yellow,
          TextAlignmentOptions.Midline,
          5000
      );
      // This tilts the text 90 degrees about X so it lies flat instead of standing upright.
      statusDisplay.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
    }

    /// <summary>
    /// Spawns connection port visuals on this structure for all input and output tiles.
    /// </summary>
    protected void SpawnConnectionPorts() {
      // With no prefab assigned, no port visuals are made; placement still completes.
      if (connectionPortPrefab == null) {
        return;
      }

      foreach (HexTile outputTile in outputTiles) {
        SpawnPort(outputTile, true);
      }

      foreach (HexTile inputTile in inputTiles) {
        SpawnPort(inputTile, false);
      }

      void SpawnPort(HexTile tile, bool isOutput) {
        ConnectionPort port = Instantiate(connectionPortPrefab, transform, false);
        port.SetPortVisual(isOutput);

        // The direction is flattened onto the local XZ plane before the port is aimed. A tile at
        // the structure's own position normalizes to zero, so the port keeps its default rotation.
        Vector3 localPos = transform.InverseTransformPoint(tile.WorldPosition);
        localPos.y = 0f;
        localPos.Normalize();
        if (localPos != Vector3.zero) {
          port.transform.localRotation = Quaternion.LookRotation(localPos, Vector3.up);
        }
      }
    }

    public override void OnNetworkDespawn() {
      base.OnNetworkDespawn();
      netInputBuffers?.Dispose();
      netOutputBuffer?.Dispose();
      netOutputBuffer.OnValueChanged = null; // Clear callbacks to avoid memory leaks
    }

    public override void OnDestroy() {
      base.OnDestroy();
      if (statusDisplay != null) {
        Destroy(statusDisplay.gameObject);
      }
    }
  }
}
