/*
 * Wraps a ushort item id as a network-serializable value type compared by number. Zero is the
 * invalid id, and default, None and INVALID_ID all hold it. Implicit conversions both ways let ids
 * mix with plain numbers.
 */
using System;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UIElements;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public struct ItemID : INetworkSerializable, IEquatable<ItemID>
    {
        public const ushort INVALID_ID = 0;
        public static readonly ItemID None = default;

        [SerializeField]
        private ushort id;
        public readonly ushort ID => id;

        public ItemID(ushort id)
        {
            this.id = id;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // Writes or reads only the ushort field.
            serializer.SerializeValue(ref id);
        }

        public override readonly string ToString() => id.ToString();

        public readonly bool Equals(ItemID other) => id == other.id;

        public override readonly int GetHashCode() => id.GetHashCode();

        public override readonly bool Equals(object obj) => obj is ItemID other && Equals(other);

        public static bool operator ==(ItemID a, ItemID b) => a.Equals(b);
        public static bool operator !=(ItemID a, ItemID b) => !a.Equals(b);
        /// <summary>
        /// Only 0 is invalid; every other value counts as valid, even one no item uses.
        /// </summary>
        public readonly bool IsValid() => id != INVALID_ID;

        public static implicit operator ushort(ItemID itemID) => itemID.id;
        public static implicit operator ItemID(ushort id) => new ItemID(id);
    }
}
