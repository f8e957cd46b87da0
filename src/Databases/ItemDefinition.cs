using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;
namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Asset wrapper that exposes one ItemData to the database.
    /// Has the purpose of wrapping <see cref="ItemData"/> so that the data-driven setup can work. In order to create new items,
    /// right click in the project file -> PlanetFactory -> Definitions -> ItemDefinition. From there, you can set the fields in the inspector.
    /// It will have you choose the database it will be stored in. To change or view the <see cref="ItemID"/>, expand the serialized reference item in the inspector.
    /// </summary>
    [CreateAssetMenu(fileName = "new ItemDefinition", menuName = "PlanetFactory/Definitions/ItemDefinition")]
    public class ItemDefinition : DatabaseValueWrapper<ItemData>
    {
        /// <summary>
        /// SerializeReference keeps the runtime subtype, such as WeaponItemData, so the subclass
        /// fields are saved with the asset.
        /// </summary>
        [SerializeReference]
        protected ItemData itemData;
        public override ItemData Value => itemData;

        /// <summary>
        /// Gives 0, the invalid id, when no data is assigned.
        /// </summary>
        public ItemID ItemID => itemData?.ItemID ?? 0;
    }
}
