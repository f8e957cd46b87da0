using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// A database used to define sub-databases of <see cref="ItemData"/>. Holds its own list of <see cref="ItemDefinition"/>.
    /// They use the derived class of <see cref="DatabaseValueWrapper{TItemData}"/>.
    /// They will stay saved in the project. They will be referenced in the main <see cref="ItemDatabase"/>. Those are the
    /// files that will actually load in game to grab necessary data.
    /// Concrete non-generic subclass, so Unity can create this sub-database as an asset.
    /// </summary>
    [CreateAssetMenu(fileName = "ItemSubDatabase", menuName = "PlanetFactory/Databases/Items/ItemSubDatabase")]
    public class ItemSubDatabase : SubDatabase<ItemData, ItemDefinition>
    {

    }
}
