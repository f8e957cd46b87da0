/*
 * Item flow contracts between tiles. A handler exposes its input tiles and takes pushed stacks,
 * returning a stack. A provider exposes its output tiles and returns a stack for a requested
 * amount.
 */
using ZenleVia.PlanetFactory.Databases;
using System.Collections.Generic;
using ZenleVia.PlanetFactory.HexSphere.Tiles;

namespace ZenleVia.PlanetFactory
{
    public interface IItemHandler
    {
        IReadOnlyList<HexTile> InputTiles { get; }
        ItemStack PushItem(ItemStack incomingStack);
    }

    public interface IItemProvider
    {
        IReadOnlyList<HexTile> OutputTiles { get; }
        ItemStack PullItem(int amount);
    }
}
