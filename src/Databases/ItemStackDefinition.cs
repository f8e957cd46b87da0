/*
 * Asset naming one item definition and a quantity, turned into an ItemStack or resolved to item
 * data through the loaded ItemDatabase.
 */
using ZenleVia.PlanetFactory.Databases;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new ItemStackDefinition", menuName = "PlanetFactory/Definitions/ItemStackDefinition")]
    public class ItemStackDefinition : ScriptableObject
    {
        [SerializeField]
        private ItemDefinition itemDef;
        public ItemID ItemID => itemDef.ItemID;

        [SerializeField]
        private int quantity = 0;
        public int Quantity => quantity;

        [System.NonSerialized]
        private ItemData _cachedData;
        /// <summary>
        /// Looked up on first read and cached; a null result is not kept, so later reads try again.
        /// </summary>
        public ItemData ItemData => _cachedData ?? (_cachedData = ItemDatabase.Instance.GetData(ItemID));

        public ItemStack ToItemStack() => new ItemStack(ItemID, Quantity);
    }
}
