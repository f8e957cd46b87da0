/*
 * Asset holding a list of item definitions with quantities, exposed as plain ItemStack values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new ItemStackDefinitionCollection", menuName = "PlanetFactory/Definitions/ItemStackDefinitionCollection")]
    public class ItemStackDefinitionCollection : ScriptableObject
    {
        [SerializeField]
        private ItemStackEntry[] itemStacks;

        [System.NonSerialized]
        private ItemStack[] _cachedStacks;
        public IReadOnlyList<ItemStack> ItemStacks
        {
            get
            {
                // Built once on first read. The cache is not serialized, so it lasts only while
                // the object is in memory, and edits to itemStacks made after that first read are
                // not reflected.
                if (_cachedStacks == null)
                {
                    _cachedStacks = new ItemStack[itemStacks.Length];
                    for (int i = 0; i < itemStacks.Length; i++)
                    {
                        // Each entry goes through the implicit ItemStack conversion below.
                        _cachedStacks[i] = itemStacks[i];
                    }
                }
                return _cachedStacks;
            }
        }

        [System.Serializable]
        public struct ItemStackEntry
        {
            public ItemDefinition itemDefinition;
            public int quantity;

            public static implicit operator ItemStack(ItemStackEntry entry)
            {
                // A missing definition, or one without item data, becomes an invalid-id stack that keeps
                // its quantity.
                return new ItemStack(entry.itemDefinition != null ? entry.itemDefinition.ItemID : ItemID.INVALID_ID, entry.quantity);
            }
        }
    }
}
