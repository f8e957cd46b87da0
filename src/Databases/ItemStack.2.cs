using Unity.Netcode;
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// An item ID with a count. Passed by value, so methods change their own copy unless they take
    /// it by ref.
    /// </summary>
    [Serializable]
    public struct ItemStack : INetworkSerializable, IEquatable<ItemStack>
    {
         /// <summary>
         /// The same value that Clear produces.
         /// </summary>
         public static readonly ItemStack Empty = new ItemStack(new ItemID(0), 0);
        [SerializeField] public ItemID itemID;
        [SerializeField] public int quantity;
        /// <summary>
        /// A stack counts as empty when its ID is 0 or its quantity is 0 or less, so (5, 0) and (0,
        /// 3) are both empty.
        /// </summary>
        public bool IsEmpty => itemID == new ItemID(0) || quantity <= 0;
        public void Clear()
        {
            itemID = new ItemID(0);
            quantity = 0;
        }

        public ItemStack(ItemID id, int qty)
        {
            itemID = id;
            quantity = qty;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // Field order sets the wire layout, and both sides must match: 2 bytes of ID, then 4
            // bytes of quantity.
            serializer.SerializeValue(ref itemID);
            serializer.SerializeValue(ref quantity);
        }
        
        /// <summary>
        /// Compares both fields exactly, so two empty stacks with different IDs or quantities are
        /// not equal. Use IsEmpty to test for emptiness.
        /// </summary>
        public readonly bool Equals(ItemStack other)
        {
            return itemID == other.itemID && quantity == other.quantity;
        }

        public override readonly int GetHashCode()
        {
            // Combines the fields as 17, then *31 + id hash, then *31 + quantity hash. For ID 2
            // and quantity 3 that gives (17 * 31 + 2) * 31 + 3 = 16402.
            int hash = 17;
            hash = hash * 31 + itemID.GetHashCode();
            hash = hash * 31 + quantity.GetHashCode();
            return hash;
        }
        
        public override readonly bool Equals(object obj)
        {
            if (obj is ItemStack other)
                return Equals(other);

            return false;
        }
        
        public static bool operator ==(ItemStack a, ItemStack b)
        {
            return a.Equals(b);
        }
        
        public static bool operator !=(ItemStack a, ItemStack b)
        {
            return !a.Equals(b);
        }
    }
}
