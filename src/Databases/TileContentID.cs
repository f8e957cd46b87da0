/*
 * Network-serializable 16-bit identifier for tile content, with 0 reserved as invalid. Equality,
 * hashing and ToString use only the ushort. Implicit conversions to and from ushort let IDs be
 * written as plain numbers.
 */
using Unity.Netcode;
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public struct TileContentID : INetworkSerializable, IEquatable<TileContentID>
    {
        public const ushort INVALID_ID = 0;
        [SerializeField] private ushort id;
        public readonly ushort ID => id;

        public TileContentID(ushort id)
        {
            this.id = id;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // The same call reads or writes depending on the serializer, which is why the field is
            // passed by ref.
            serializer.SerializeValue(ref id);
        }

        public override readonly string ToString()
        {
            return id.ToString();
        }

        public readonly bool Equals(TileContentID other) => id == other.id;

        public override readonly int GetHashCode() => id.GetHashCode();

        public override readonly bool Equals(object obj)
        {
            if (obj is TileContentID other)
                return Equals(other);

            return false;
        }

        public static bool operator ==(TileContentID a, TileContentID b) => a.Equals(b);

        public static bool operator !=(TileContentID a, TileContentID b) => !a.Equals(b);

        /// <summary>
        /// Only 0 is invalid, so default(TileContentID) counts as invalid.
        /// </summary>
        public readonly bool IsValid()
        {
            return id != INVALID_ID;
        }

        public static implicit operator ushort(TileContentID structureID) => structureID.id;
        /// <summary>
        /// Every ushort converts, including 0, so a converted value may still need an IsValid
        /// check.
        /// </summary>
        public static implicit operator TileContentID(ushort id) => new TileContentID(id);
    }
}
