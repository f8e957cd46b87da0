/*
 * Gives item stacks value semantics. Clear resets a stack to no item and zero quantity. The object
 * Equals override and both operators route to the typed Equals(ItemStack) overload, so every
 * equality path agrees.
 */
using Unity.Netcode;
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    public partial struct ItemStack : INetworkSerializable, IEquatable<ItemStack>
    {
        public void Clear()
        {
            itemID = ItemID.None;
            quantity = 0;
        }

        /// <summary>
        /// Mixes both fields with the 17 and 31 multiply-and-add pattern, so stacks that differ in
        /// item or quantity usually hash apart. In an unchecked context, overflow simply wraps.
        /// </summary>
        public override readonly int GetHashCode()
        {
            int hash = 17;
            hash = hash * 31 + itemID.GetHashCode();
            hash = hash * 31 + quantity.GetHashCode();
            return hash;
        }
        
        public override readonly bool Equals(object obj)
        {
            // Null and boxed values of other types fall through to false.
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
