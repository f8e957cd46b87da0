/*
 * Pairs an item id with a count as a value type that Netcode can send and that compares by both
 * fields. An empty stack may still carry an id, which Empty(itemID) and WithQuantity rely on.
 */
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UIElements;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Defines a stack of items with an <see cref="ItemID"/> and quantity. 
    /// </summary>
    [System.Serializable]
    public partial struct ItemStack : INetworkSerializable, System.IEquatable<ItemStack>
    {
        public ItemID itemID;
        public int quantity;

        /// <summary>
        /// Either condition empties a stack: id 5 with quantity 0 and id 0 with quantity 3 both
        /// count as empty.
        /// </summary>
        public readonly bool IsEmpty => quantity <= 0 || itemID == ItemID.INVALID_ID;

        public ItemStack(ItemID itemID, int quantity)
        {
            this.itemID = itemID;
            this.quantity = quantity;
        }

        public static ItemStack Empty() => new ItemStack(ItemID.INVALID_ID, 0);

        public static ItemStack Empty(ItemID itemID) => new ItemStack(itemID, 0);

        public readonly ItemStack WithQuantity(int newQuantity) => new ItemStack(itemID, newQuantity);

        public readonly bool IsValid() => itemID.IsValid();

        public readonly bool Equals(ItemStack other) => itemID == other.itemID && quantity == other.quantity;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // Both ends must read and write in this order, id first and then quantity.
            serializer.SerializeValue(ref itemID);
            serializer.SerializeValue(ref quantity);
        }
    }
}
