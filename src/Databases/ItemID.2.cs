using Unity.Netcode;
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Network-serializable item ID. Value 0 is reserved as invalid and marks empty stacks.
    /// </summary>
    [Serializable]
    public struct ItemID : INetworkSerializable, IEquatable<ItemID>
    {
        public const ushort INVALID_ID = 0;
        [SerializeField] private ushort id;
        public readonly ushort ID => id;

        public ItemID(ushort id)
        {
            this.id = id;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // Written as one ushort (2 bytes), so valid IDs run from 1 to 65535.
            serializer.SerializeValue(ref id);
        }

        public override readonly string ToString()
        {
            return id.ToString();
        }

        /// <summary>
        /// Equality and hash use only the number, so the ID works as a dictionary key.
        /// </summary>
        public readonly bool Equals(ItemID other) => id == other.id;

        public override readonly int GetHashCode() => id.GetHashCode();

        public override readonly bool Equals(object obj)
        {
            if (obj is ItemID other)
                return Equals(other);

            return false;
        }

        public static bool operator ==(ItemID a, ItemID b) => a.Equals(b);

        public static bool operator !=(ItemID a, ItemID b) => !a.Equals(b);

        public readonly bool IsValid()
        {
            return id != INVALID_ID;
        }

        /// <summary>
        /// Implicit conversions both ways let ushort values stand in for ItemID in calls and
        /// comparisons.
        /// </summary>
        public static implicit operator ushort(ItemID itemID) => itemID.id;
        public static implicit operator ItemID(ushort id) => new ItemID(id);
    }
}
