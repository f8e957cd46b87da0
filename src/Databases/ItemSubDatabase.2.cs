using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Concrete non-generic subclass, so Unity can create this sub-database as an asset.
    /// </summary>
    [CreateAssetMenu(fileName = "ItemSubDatabase", menuName = "PlanetFactory/Databases/Items/ItemSubDatabase")]
    public class ItemSubDatabase : SubDatabase<ItemData, ItemDefinition>
    {
        
    }
}
