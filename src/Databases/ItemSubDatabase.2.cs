using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Concrete non-generic subclass, so Unity can create this sub-database as an asset.
    /// </summary>
    public partial class ItemSubDatabase : SubDatabase<ItemData, ItemDefinition>
    {
        
    }
}
