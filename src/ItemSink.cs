using ZenleVia.PlanetFactory.Databases;
using TMPro;
using UnityEngine;

namespace ZenleVia.PlanetFactory {
  /// <summary>
  /// Structure that accepts all incoming items and discards them.
  /// </summary>
  public class ItemSink : IOStructure {
    public override int InputTileCount => 1;
    public override int OutputTileCount => 0; // Sink has no output tiles
    /// <summary>
    /// Everything is accepted and discarded, even before spawn; nothing is ever buffered.
    /// </summary>
    public override ItemStack PushItem(ItemStack incomingStack) => ItemStack.Empty();
  }
}
